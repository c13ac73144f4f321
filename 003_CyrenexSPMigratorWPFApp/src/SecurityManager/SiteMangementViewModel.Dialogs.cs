using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddUserDialog;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CheckPermissionsDialog;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.InheritanceCheckDialog;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SetUpDefaultGroupsDialog;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// The dialogs the groups panes ask for: a pane publishes a WebPermissionOperationsMessage
    /// (check, grant, remove, inherit, break, compare inheritance) or a PermissionsMessage (one group's
    /// row menu, or the pane's Edit Permissions); the screen opens the dialog on the pane's site (or,
    /// on a list's pane, its list) and reloads the pane after it.
    /// </summary>
    public partial class SiteMangementViewModel : IHandle<WebPermissionOperationsMessage>, IHandle<PermissionsMessage>
    {
        private readonly SMSession _session = new SMSession();

        /// <summary>The pane a message came from: the list's pane when it names a list, else the site's.</summary>
        private GroupsViewModel PaneOf(string listId)
        {
            if (!string.IsNullOrEmpty(listId) && ListPermissionsView is GroupsViewModel listPane && listPane.ListId == listId)
                return listPane;
            return ManageView?.GroupsView;
        }

        private static List<string> SiteCollectionUrls(Resource resource)
        {
            return new List<string> { string.IsNullOrEmpty(resource.SiteCollectionUrl) ? resource.SiteUrl : resource.SiteCollectionUrl };
        }

        /// <summary>
        /// The site-level buttons of a pane. The inherit/break buttons follow their labels: on a site
        /// (or list) with its own permissions Inherit Permissions drops them (after a confirmation);
        /// on an inheriting one the same button reads Break With Permissions (copy the parent's) and
        /// the other one, which sends BreakWithPermissions, reads Break Without Permissions (start
        /// empty; a site then sets up its default groups). Nothing a dialog or the service throws
        /// leaves the handler.
        /// </summary>
        public async void Handle(WebPermissionOperationsMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            var pane = PaneOf(message.ListId);
            var resource = pane?.SelectedSite;
            if (resource == null)
                return;
            try
            {
                await RunOperation(message, pane, resource);
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        private async Task RunOperation(WebPermissionOperationsMessage message, GroupsViewModel pane, Resource resource)
        {
            switch (message.Operation)
            {
                case WebPermissionOperations.CheckPermissions:
                case WebPermissionOperations.CheckPermissionsGrant:
                    await OpenDialog(new Dialogs.CheckPermissionsDialog.CheckPermissionDialogViewModel(_migrationBaseFactory, _eventAggregator, resource, _connection, ViewModelId, SiteCollectionUrls(resource)));
                    break;
                case WebPermissionOperations.RemovePermissions:
                    if (await OpenDialog(new Dialogs.RemoveWebPermissionsDialogViewModel(_migrationBaseFactory, _eventAggregator, resource, _connection, message.SecurityGroups)))
                        await ReloadPane(pane);
                    break;
                case WebPermissionOperations.InheritanceCheck:
                    await OpenDialog(new InheritanceCheckDialogViewModel(_migrationBaseFactory, _eventAggregator, resource, _connection, ViewModelId));
                    break;
                case WebPermissionOperations.InheritPermissions:
                    if (pane.HasUniquePermission)
                        await InheritFromParent(pane, resource);
                    else
                        await BreakInheritance(pane, resource, true);
                    break;
                case WebPermissionOperations.BreakWithPermissions:
                case WebPermissionOperations.BreakWithOutPermissions:
                    await BreakInheritance(pane, resource, false);
                    break;
                case WebPermissionOperations.GrantPermissions:
                    var grant = new Dialogs.GrantPermissionsDialog.GrantPermissionsDialogViewModel(_migrationBaseFactory, _eventAggregator, resource, _connection, ViewModelId,
                        SiteTreeViewModel, Dialogs.GrantPermissionVMFrom.SiteOrListPermissionsVM, !string.IsNullOrEmpty(message.ListId)) { PopupTitle = Constant.GrantPermissions, DialogManager = _dialogManager };
                    await grant.GrantPermissionViewModel.GetPermissionLevels();
                    if (await OpenDialog(grant))
                        await ReloadPane(pane);
                    break;
                default:
                    _migrationBaseFactory.MigrationConfig.Logger?.LogInfoMessage($"Security Manager: '{message.Operation}' has no dialog yet.");
                    break;
            }
        }

        /// <summary>
        /// A group row's menu: Add User picks users and adds them to the group; View Permissions
        /// checks where the group has permissions; Group Settings changes the group's settings and
        /// levels; Edit Permissions (a row's, or the pane's button on the selected rows) changes the
        /// levels the users and groups hold.
        /// </summary>
        public async void Handle(PermissionsMessage message)
        {
            if (message.ViewModelId != ViewModelId)
                return;
            var pane = PaneOf(message.ListId);
            var resource = pane?.SelectedSite;
            if (resource == null)
                return;
            try
            {
                await RunAction(message, pane, resource);
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        private async Task RunAction(PermissionsMessage message, GroupsViewModel pane, Resource resource)
        {
            switch (message.PermissionAction)
            {
                case PermissionAction.AddUser:
                    if (message.SecurityGroup?.PermissionInfo?.Member is SMGroup group)
                        await AddUsersToGroup(pane, message.SecurityGroup, group, resource);
                    break;
                case PermissionAction.ViewPermission:
                    if (message.SecurityGroup?.PermissionInfo?.Member != null)
                    {
                        var check = new Dialogs.CheckPermissionsDialog.CheckPermissionDialogViewModel(_migrationBaseFactory, _eventAggregator, resource, _connection, ViewModelId, SiteCollectionUrls(resource));
                        check.PeoplePicker.SelectedItems.Add(message.SecurityGroup.PermissionInfo.Member);
                        check.CheckPermissions();
                        await OpenDialog(check);
                    }
                    break;
                case PermissionAction.GroupSettings:
                    if (message.SecurityGroup?.PermissionInfo?.Member is SMGroup)
                        await OpenGroupSettings(pane, message, new List<SKMRoleAssignment> { message.SecurityGroup.PermissionInfo }, false,
                            string.Format(Constant.GroupSettingsHeader, message.SecurityGroup.GroupName));
                    break;
                case PermissionAction.EditPermission:
                    // A row's menu edits that row; the pane's Edit Permissions button, the selected rows.
                    var rows = message.SecurityGroup != null ? new List<SecurityGroup> { message.SecurityGroup } : message.SecurityGroups ?? new List<SecurityGroup>();
                    var assignments = rows.Where(r => r.PermissionInfo?.Member != null).Select(r => r.PermissionInfo).ToList();
                    if (assignments.Count > 0)
                        await OpenGroupSettings(pane, message, assignments, true,
                            string.Format(Constant.EditPermissionsTitle, string.Join(", ", assignments.Select(a => a.Member.Name))));
                    else
                    {
                        _session.Add(NotificationType.Information, "Select the users or groups whose permissions to edit.", Constant.EditPermissions, null);
                        _session.Show();
                    }
                    break;
                default:
                    _migrationBaseFactory.MigrationConfig.Logger?.LogInfoMessage($"Security Manager: '{message.PermissionAction}' has no dialog yet.");
                    break;
            }
        }

        /// <summary>
        /// The group settings dialog on role assignments: a group's settings and levels, or
        /// (permissionsOnly) only the levels the users and groups hold. The pane reloads after it.
        /// </summary>
        private async Task OpenGroupSettings(GroupsViewModel pane, PermissionsMessage message, List<SKMRoleAssignment> assignments, bool permissionsOnly, string title)
        {
            var dialog = new Dialogs.GroupSettingsDialog.GroupSettingsDialogViewModel(_migrationBaseFactory, _eventAggregator, assignments, _connection, pane.ViewModelId,
                Dialogs.CreateGroupVMFrom.GroupSettings, SiteTreeViewModel.SelectedResourceNodes, !string.IsNullOrEmpty(message.ListId)) { PopupTitle = title, DialogManager = _dialogManager };
            dialog.CreateGroupViewModel.IsPermissionsOnly = permissionsOnly;
            await dialog.GetPermissions();
            await OpenDialog(dialog);
            await ReloadPane(pane);
        }

        private async Task AddUsersToGroup(GroupsViewModel pane, SecurityGroup row, SMGroup group, Resource resource)
        {
            var dialog = new AddUserDialogViewModel(_migrationBaseFactory, _eventAggregator, row, SiteCollectionUrls(resource), _connection, ViewModelId);
            if (!await OpenDialog(dialog))
                return;
            var config = _migrationBaseFactory.MigrationConfig;
            var users = dialog.PeoplePicker.SelectedItems.OfType<SMUser>().ToList();
            try
            {
                _session.CreateReport(config, SecurityActionType.AddMembers, SecuritySessionType.CustomizePermissions);
                bool done;
                using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                    done = await securityManager.AddUsersToGroups(_connection, users, new List<SMGroup> { group });
                if (done)
                    _session.Add(NotificationType.Information, SMNotificationMessages.SuccessAddUserToGroups, "Add User(s)", new OpenSMReportsMessage { SecuritySessionReport = config.SecurityMangerReport });
                else
                    _session.Add(NotificationType.Error, SMNotificationMessages.ErrorAddUserToGroups, "Add User(s)", new OpenSMReportsMessage { SecuritySessionReport = config.SecurityMangerReport });
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex);
                _session.Add(NotificationType.Error, SMNotificationMessages.ErrorAddUserToGroups, "Add User(s)", null);
            }
            finally
            {
                _session.UpdateReport(config);
                _session.Show();
            }
            await ReloadPane(pane);
        }

        /// <summary>The lists ticked on the lists tab can be given permissions together.</summary>
        public bool CanGrantPermissions => _selectedLists.Count > 0;

        /// <summary>Grant Permissions on the lists ticked on the manage pane's lists tab; the lists reload after it.</summary>
        public async void GrantPermissions()
        {
            var site = ManageView?.SelectedSite;
            if (site == null || _selectedLists.Count == 0)
                return;
            try
            {
                var lists = _selectedLists.Select(l => new SMResource
                {
                    Title = l.Name, Url = l.Url, SiteUrl = l.SiteUrl, SPSiteObject = l.NodeType,
                    SiteCollectionUrl = string.IsNullOrEmpty(l.SiteCollectionUrl) ? l.SiteUrl : l.SiteCollectionUrl
                }).ToList();
                var grant = new Dialogs.GrantPermissionsDialog.GrantPermissionsDialogViewModel(_migrationBaseFactory, _eventAggregator, site, _connection, ViewModelId,
                    SiteTreeViewModel, Dialogs.GrantPermissionVMFrom.UniquePermissionsVM, true, lists) { PopupTitle = Constant.GrantPermissions, DialogManager = _dialogManager };
                await grant.GrantPermissionViewModel.GetPermissionLevels();
                if (await OpenDialog(grant))
                    await ManageView.GetLists();
            }
            catch (Exception ex)
            {
                _migrationBaseFactory?.MigrationConfig?.Logger?.LogException(ex);
            }
        }

        /// <summary>Drops the site's own permissions once the user confirms.</summary>
        private async Task InheritFromParent(GroupsViewModel pane, Resource resource)
        {
            var confirm = new ConfirmDialogViewModel(SKConstant.Confirm, $"You are about to inherit permissions from the parent site. Any custom permissions of '{resource.Name}' will be lost. Continue?", 80);
            if (await _dialogManager.ShowModalPopup(confirm, this) != MetroDialogResult.Ok)
                return;
            await RunInheritance(pane, resource, "Inherit Permissions", s => s.ResetRoleInheritance(_connection, resource.SiteUrl, pane.GetListId(pane.ListId)));
        }

        /// <summary>
        /// Stops inheriting: with copyRoleAssignments the parent's permissions become the site's own;
        /// without, the site starts empty and the default groups dialog follows.
        /// </summary>
        private async Task BreakInheritance(GroupsViewModel pane, Resource resource, bool copyRoleAssignments)
        {
            string title = copyRoleAssignments ? "Break With Permissions" : "Break Without Permissions";
            if (!await RunInheritance(pane, resource, title, s => s.BreakRoleInheritance(_connection, resource.SiteUrl, copyRoleAssignments, pane.GetListId(pane.ListId))))
                return;
            // A list starts empty; default groups are a site's.
            if (!copyRoleAssignments && string.IsNullOrEmpty(pane.ListId))
            {
                await OpenDialog(new SetUpDefaultGroupsDialogViewModel(_migrationBaseFactory, _eventAggregator, new List<Resource> { resource }, _connection, ViewModelId,
                    WebPermissionOperations.BreakWithOutPermissions, SiteCollectionUrls(resource)));
                await ReloadPane(pane);
            }
        }

        private async Task<bool> RunInheritance(GroupsViewModel pane, Resource resource, string title, Func<ISecurityManager, Task<bool>> action)
        {
            var config = _migrationBaseFactory.MigrationConfig;
            bool done = false;
            try
            {
                using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                    done = await action(securityManager);
                if (done)
                    _session.Add(NotificationType.Information, $"{title}: '{resource.Name}' updated.", title, null);
                else
                    _session.Add(NotificationType.Error, $"{title}: '{resource.Name}' could not be changed.", title, null);
            }
            catch (Exception ex)
            {
                config.Logger?.LogException(ex);
                _session.Add(NotificationType.Error, $"{title}: '{resource.Name}' could not be changed.", title, null);
            }
            _session.Show();
            await ReloadPane(pane);
            return done;
        }

        /// <summary>Reads the site's (or the pane's list's) inheritance again and reloads the pane's rows and buttons.</summary>
        private async Task ReloadPane(GroupsViewModel pane)
        {
            try
            {
                if (string.IsNullOrEmpty(pane.ListId))
                    await pane.GetCurrentWebPermissions();
                else
                    using (ISecurityManager securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                        pane.SelectedSite.HasUniquePermission = (await securityManager.GetLists(_connection, pane.SelectedSite.SiteUrl))
                            .FirstOrDefault(l => l.Id == pane.GetListId(pane.ListId))?.HasUniqueRoleAssignments;
                await pane.UpdateButtonNames(pane.ListId);
            }
            catch (Exception ex)
            {
                _migrationBaseFactory.MigrationConfig.Logger?.LogException(ex);
            }
        }
    }
}
