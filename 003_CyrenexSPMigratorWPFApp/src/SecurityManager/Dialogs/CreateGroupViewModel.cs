/*
 * The constructor decides the mode: role assignments with members mean edit mode, and the first
 * SMGroup among them fills in the form. GetPermissions loads the levels of the first site and
 * preselects the ones already held. StartGroupSettings either creates the group on each site and
 * grants its levels (on the site, or on lists and items, as the flags say), or, in edit mode,
 * updates each group and replaces its levels when the chosen set differs. DeleteGroups removes the
 * edited groups site by site after the user confirms. Every action goes through dialogBase for
 * busy state, report and notifications, publishes GroupPermissionsUpdatedMessage tagged with
 * _parentId, and may end with Proceed.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Creates a SharePoint group on the chosen sites (its name, description, owner, membership
    /// settings and the permission levels it gets), or, opened on a group's role assignments,
    /// changes that group's settings and levels or deletes it. The dialog it sits in
    /// (dialogBase) carries the busy state, the report and the notifications; a dialog opened for
    /// its Create Group button ends with the new groups, as grant choices, for its opener.
    /// </summary>
    public class CreateGroupViewModel : Screen
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;
        private readonly List<SKMRoleAssignment> _roleAssignments;
        private readonly Connection _connection;
        private readonly Guid _parentId;
        private readonly SecurityManagerDialogBase _dialogBase;
        /// <summary>
        /// This value picks where SiteUrls reads its sites from when there are no role assignments.
        /// </summary>
        private readonly CreateGroupVMFrom _openedFrom;
        private readonly List<ResourceNode> _selectedSites;
        private readonly bool _isListLevel;
        /// <summary>
        /// This may be null: SiteUrls and the list-level grant both guard against that.
        /// </summary>
        private readonly List<SMResource> _smResources;

        private string groupName, groupDescription;
        /// <summary>
        /// OnlyAllowMembersViewMembership starts as true for a new group; an edited group
        /// overwrites it in the constructor.
        /// </summary>
        private bool onlyAllowMembersViewMembership = true, allowMembersEditMembership, allowRequestToJoinLeave, autoAcceptRequestToJoinLeave;
        private string requestToJoinLeaveEmailSetting;
        private ObservableCollection<MultiSelectComboBoxItem> permissions, selectedPermissions;
        private bool isListLibrarySelected, isItemsSelected, showNameError, showPermissionError;

        public CreateGroupViewModel(IMigrationBaseFactory migrationBaseFactory, List<SKMRoleAssignment> roleAssignments, Connection connection, Guid parentId,
            SecurityManagerDialogBase dialogBase, CreateGroupVMFrom createGroupVMOpenedFrom, List<ResourceNode> selectedSites = null, bool isListLevel = false,
            List<SMResource> smResources = null)
        {
            _migrationBaseFactory = migrationBaseFactory;
            // IsEditMode and SiteUrls both depend on this count, so null is treated as no
            // assignments.
            _roleAssignments = roleAssignments ?? new List<SKMRoleAssignment>();
            _connection = connection;
            _parentId = parentId;
            _dialogBase = dialogBase;
            _openedFrom = createGroupVMOpenedFrom;
            _selectedSites = selectedSites ?? new List<ResourceNode>();
            _isListLevel = isListLevel;
            _smResources = smResources;
            // The picker's sites are computed once here, so it searches the same sites the group
            // is saved on.
            OwnerPicker = new PeoplePicker(migrationBaseFactory, connection, SiteUrls(), false, PrincipalType.All);
            // Assignments with a null member are dropped, so assignments without members leave the
            // dialog in create mode.
            UserActionsDataGrid = new BindableCollection<SMPrincipal>(_roleAssignments.Select(r => r.Member).Where(m => m != null));
            SelectedPermissions = new ObservableCollection<MultiSelectComboBoxItem>();
            // Only the first group fills the form. When several groups are edited, saving applies
            // this one form to all of them.
            var group = UserActionsDataGrid.OfType<SMGroup>().FirstOrDefault();
            if (group != null)
            {
                GroupName = group.Name;
                GroupDescription = group.Description;
                OnlyAllowMembersViewMembership = group.OnlyAllowMembersViewMembership;
                AllowMembersEditMembership = group.AllowMembersEditMembership;
                AllowRequestToJoinLeave = group.AllowRequestToJoinLeave;
                AutoAcceptRequestToJoinLeave = group.AutoAcceptRequestToJoinLeave;
                RequestToJoinLeaveEmailSetting = group.RequestToJoinLeaveEmailSetting;
                if (group.Owner != null)
                    OwnerPicker.SelectedItems.Add(group.Owner);
            }
        }

        /// <summary>Opened on a group's role assignments: it changes that group instead of making one.</summary>
        public bool IsEditMode => UserActionsDataGrid.Count > 0;

        /// <summary>The groups (or, editing permissions, the users and groups) being changed: name and site collection.</summary>
        public BindableCollection<SMPrincipal> UserActionsDataGrid { get; }

        /// <summary>Only the levels the role assignments hold change (Edit Permissions), not a group's settings.</summary>
        public bool IsPermissionsOnly { get; set; }

        public PeoplePicker OwnerPicker { get; }

        public bool IsFromGrantPermissionView { get; set; }

        public bool IsFromCreateGrpBtn { get; set; }

        public string GroupName { get => groupName; set { groupName = value; NotifyOfPropertyChange(() => GroupName); } }
        public string GroupDescription { get => groupDescription; set { groupDescription = value; NotifyOfPropertyChange(() => GroupDescription); } }
        public bool OnlyAllowMembersViewMembership { get => onlyAllowMembersViewMembership; set { onlyAllowMembersViewMembership = value; NotifyOfPropertyChange(() => OnlyAllowMembersViewMembership); } }
        public bool AllowMembersEditMembership { get => allowMembersEditMembership; set { allowMembersEditMembership = value; NotifyOfPropertyChange(() => AllowMembersEditMembership); } }
        public bool AllowRequestToJoinLeave { get => allowRequestToJoinLeave; set { allowRequestToJoinLeave = value; NotifyOfPropertyChange(() => AllowRequestToJoinLeave); } }
        public bool AutoAcceptRequestToJoinLeave { get => autoAcceptRequestToJoinLeave; set { autoAcceptRequestToJoinLeave = value; NotifyOfPropertyChange(() => AutoAcceptRequestToJoinLeave); } }
        public string RequestToJoinLeaveEmailSetting { get => requestToJoinLeaveEmailSetting; set { requestToJoinLeaveEmailSetting = value; NotifyOfPropertyChange(() => RequestToJoinLeaveEmailSetting); } }
        public bool ShowNameError { get => showNameError; set { showNameError = value; NotifyOfPropertyChange(() => ShowNameError); } }
        public bool ShowPermissionError { get => showPermissionError; set { showPermissionError = value; NotifyOfPropertyChange(() => ShowPermissionError); } }

        /// <summary>The levels the group may get; null until GetPermissions has run.</summary>
        public ObservableCollection<MultiSelectComboBoxItem> Permissions { get => permissions; set { permissions = value; NotifyOfPropertyChange(() => Permissions); } }

        public ObservableCollection<MultiSelectComboBoxItem> SelectedPermissions { get => selectedPermissions; set { selectedPermissions = value; NotifyOfPropertyChange(() => SelectedPermissions); } }

        /// <summary>The grant reaches the sites' lists (and, with IsItemsSelected, their items) as well.</summary>
        public bool IsListLibrarySelected { get => isListLibrarySelected; set { isListLibrarySelected = value; NotifyOfPropertyChange(() => IsListLibrarySelected); } }
        public bool IsItemsSelected { get => isItemsSelected; set { isItemsSelected = value; NotifyOfPropertyChange(() => IsItemsSelected); } }

        /// <summary>The sites the group is made on: the edited group's site, else the chosen resources.</summary>
        private List<string> SiteUrls()
        {
            IEnumerable<string> urls;
            // The precedence is: role assignments (member's site collection, else the assignment's
            // site), then resources for the unique-permissions origins (SiteUrl, else Url), then
            // the chosen nodes' sites.
            if (_roleAssignments.Count > 0)
                urls = _roleAssignments.Select(r => string.IsNullOrEmpty(r.Member?.SiteCollectionUrl) ? r.SiteUrl : r.Member.SiteCollectionUrl);
            else if (_openedFrom == CreateGroupVMFrom.UniquePermissionsVM || _openedFrom == CreateGroupVMFrom.UniquePermissionsVMThroughCreateBtn || _openedFrom == CreateGroupVMFrom.UniquePermissionsGroupSettingsVM)
                urls = (_smResources ?? new List<SMResource>()).Select(r => string.IsNullOrEmpty(r.SiteUrl) ? r.Url : r.SiteUrl);
            else
                urls = _selectedSites.Where(n => n?.Resource != null).Select(n => n.Resource.SiteUrl);
            // Empty entries are dropped and case-insensitive duplicates removed, keeping
            // first-seen order, so FirstOrDefault in GetPermissions gets the earliest site.
            return urls.Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Loads the first site's permission levels; an edited group's current levels start chosen.</summary>
        public async Task GetPermissions()
        {
            // Only the first site's levels are offered. The level objects chosen from it are the
            // ones passed for every site during creation.
            var siteUrl = SiteUrls().FirstOrDefault();
            // With no site, Permissions stays null.
            if (siteUrl == null)
                return;
            try
            {
                List<SMPermissionLevel> levels;
                using (var securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                    levels = await securityManager.GetPermissionLevels(_connection, siteUrl);
                // The Id joins the level ID and its site URL, so equal IDs from different sites
                // stay apart.
                Permissions = new ObservableCollection<MultiSelectComboBoxItem>(levels.Select(l => new MultiSelectComboBoxItem { DataItem = l, Id = l.ID + l.SiteUrl }));
                // Level names held by all the assignments are pooled and matched to this site's
                // levels by name, ignoring case.
                var held = _roleAssignments.SelectMany(r => r.RoleDefinitions ?? new List<string>()).ToList();
                SelectedPermissions = new ObservableCollection<MultiSelectComboBoxItem>(Permissions.Where(p => held.Contains(((SMPermissionLevel)p.DataItem).Name, StringComparer.OrdinalIgnoreCase)));
            }
            catch (Exception ex)
            {
                _dialogBase.NotifyError(ex, "Unable to read the permission levels.", "Group Settings");
                _dialogBase.ShowNotification();
            }
        }

        private List<SMPermissionLevel> ChosenLevels()
        {
            // A null selection counts as empty, and only items carrying an SMPermissionLevel are
            // kept.
            return (SelectedPermissions ?? new ObservableCollection<MultiSelectComboBoxItem>()).Select(p => p.DataItem).OfType<SMPermissionLevel>().ToList();
        }

        private SMGroup GroupFromForm()
        {
            return new SMGroup
            {
                Name = GroupName?.Trim(),
                Title = GroupName?.Trim(),
                Description = GroupDescription,
                Owner = OwnerPicker.SelectedItems.FirstOrDefault(),
                PrincipalType = PrincipalType.Group,
                OnlyAllowMembersViewMembership = OnlyAllowMembersViewMembership,
                AllowMembersEditMembership = AllowMembersEditMembership,
                AllowRequestToJoinLeave = AllowRequestToJoinLeave,
                AutoAcceptRequestToJoinLeave = AutoAcceptRequestToJoinLeave,
                RequestToJoinLeaveEmailSetting = RequestToJoinLeaveEmailSetting
            };
        }

        /// <summary>A group needs a name and, when it is made, at least one level.</summary>
        private bool IsValid()
        {
            // A name is needed unless only permissions are being changed.
            ShowNameError = !IsPermissionsOnly && string.IsNullOrWhiteSpace(GroupName);
            // Levels are needed only when creating. In edit mode an empty choice is allowed, and
            // it strips every held level in StartGroupSettings.
            ShowPermissionError = !IsEditMode && ChosenLevels().Count == 0;
            return !ShowNameError && !ShowPermissionError;
        }

        /// <summary>Creates the group on each site, or saves the edited group's settings and levels.</summary>
        public async void StartGroupSettings()
        {
            if (!IsValid())
                return;
            // The title and the report's action type use the same precedence: permissions-only,
            // then edit, then create.
            string title = IsPermissionsOnly ? Constant.EditPermissions : IsEditMode ? "Group Settings" : "Create Group";
            var config = _migrationBaseFactory.MigrationConfig;
            var created = new List<SMPermissionLevel>();
            bool success = true;
            try
            {
                _dialogBase.IsBusy = true;
                _dialogBase.InitializeCancellationToken();
                // The report is opened before any change; the finally block updates it whatever
                // happens.
                await _dialogBase.CreateReport(IsPermissionsOnly ? SecurityActionType.GRANT_PERMISSION : IsEditMode ? SecurityActionType.GroupSettings : SecurityActionType.CreateGroup, SecuritySessionType.CustomizePermissions);
                var levels = ChosenLevels();
                // The "Lists and libraries" and "Items" boxes, for a new group's levels as for an edit.
                var options = new SMOptions { CanIncludeLists = IsListLibrarySelected, CanIncludeItems = IsItemsSelected };
                using (var securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    if (IsEditMode)
                    {
                        // Only group members are changed, unless permissions-only, which takes
                        // every member, users included.
                        foreach (var assignment in _roleAssignments.Where(r => r.Member is SMGroup || (IsPermissionsOnly && r.Member != null)))
                        {
                            SMPrincipal principal = assignment.Member;
                            if (!IsPermissionsOnly)
                            {
                                var group = GroupFromForm();
                                // The form's group takes the assignment's Id so the update targets
                                // the existing group. The updated object is then the one granted
                                // levels.
                                group.Id = assignment.Member.Id;
                                // Failures are combined with &=: one false call makes success
                                // false, but later assignments still run.
                                success &= await securityManager.UpdateGroup(_connection, assignment.SiteUrl, group);
                                principal = group;
                            }
                            var held = assignment.RoleDefinitions ?? new List<string>();
                            var names = levels.Select(l => l.Name).ToList();
                            // The comparison ignores order and case but counts duplicates. Held
                            // {"Read","Edit"} against chosen {"edit","read"} is equal, so nothing
                            // is removed or granted.
                            if (!held.OrderBy(n => n).SequenceEqual(names.OrderBy(n => n), StringComparer.OrdinalIgnoreCase))
                            {
                                // When the sets differ, all held levels are removed here and the
                                // chosen ones granted back below, instead of adding or removing
                                // one at a time.
                                success &= await securityManager.RemoveRoleAssignments(_connection, assignment.SiteUrl, new List<SKMRoleAssignment> { assignment }, true);
                                // The boxes take the levels not kept off where the new ones go: the site's lists and items with their own
                                // permissions, or, on a list's row, that list's items with their own permissions.
                                if (IsListLibrarySelected || IsItemsSelected)
                                    success &= await securityManager.RemovePermissions(_connection, new List<SMResource> { string.IsNullOrEmpty(assignment.ListUrl)
                                            ? new SMResource { Url = assignment.SiteUrl, SiteUrl = assignment.SiteUrl }
                                            : new SMResource { Url = assignment.ListUrl, SiteUrl = assignment.SiteUrl, Title = assignment.ListTitle, SPSiteObject = SharePointSiteObject.List } },
                                        new List<SMPrincipal> { principal }, held.Except(names, StringComparer.OrdinalIgnoreCase).Select(n => new SMPermissionLevel { Name = n }).ToList(), false, options);
                                // An assignment read on a list (ListUrl) gets its levels back on that list.
                                if (levels.Count > 0)
                                    success &= await securityManager.GrantPermission(_connection, assignment.SiteUrl, new List<SMPrincipal> { principal }, levels, true, options,
                                        string.IsNullOrEmpty(assignment.ListUrl) ? null : new Resource(assignment.SPSiteObject) { Url = assignment.ListUrl, SiteUrl = assignment.SiteUrl });
                            }
                        }
                    }
                    else
                    {
                        foreach (var siteUrl in SiteUrls())
                        {
                            // Cancellation is checked before each site while creating. The edit
                            // path has no such check.
                            config.CancellationToken.ThrowIfCancellationRequested();
                            // At list level the web only holds the group: its levels go where Grant there puts them, on the lists the
                            // dialog was opened for (the lists tab's ticked ones, else the picked list) and, with Items, on their items
                            // with their own permissions.
                            var group = await securityManager.CreateGroup(_connection, siteUrl, GroupFromForm(), _isListLevel ? null : levels);
                            var principals = new List<SMPrincipal> { group };
                            // Resources are matched to this site by their SiteUrl, else their Url,
                            // ignoring case, so each site grants only on its own lists.
                            if (_isListLevel && _smResources?.Count > 0)
                                success &= await securityManager.GrantPermissions(_connection, _smResources.Where(r => string.Equals(string.IsNullOrEmpty(r.SiteUrl) ? r.Url : r.SiteUrl, siteUrl, StringComparison.OrdinalIgnoreCase)).ToList(),
                                    principals, true, levels, options);
                            else if (_isListLevel)
                                foreach (var list in _selectedSites.Where(n => n?.Resource != null && string.Equals(n.Resource.SiteUrl, siteUrl, StringComparison.OrdinalIgnoreCase)).Select(n => n.Resource).ToList())
                                    success &= await securityManager.GrantPermission(_connection, siteUrl, principals, levels, true, options, list);
                            // As Grant does, the boxes also give the group its levels on the site's lists and items with their own permissions.
                            else if (IsListLibrarySelected || IsItemsSelected)
                                success &= await securityManager.GrantPermission(_connection, siteUrl, principals, levels, true, options, null);
                            // Each new group becomes a grant choice: its Id 7 gives the ID
                            // "group:7", with the GROUP site object and the site it was made on.
                            created.Add(new SMPermissionLevel { ID = "group:" + group.Id, Name = group.Name, Description = group.Description, SPSiteObject = SharePointSiteObject.GROUP, SiteUrl = siteUrl });
                        }
                    }
                }
                if (success)
                    _dialogBase.NotifySuccess(IsPermissionsOnly ? "The permissions were changed." : IsEditMode ? $"The settings of '{GroupName}' were saved." : $"The group '{GroupName}' was created.", title,
                        new OpenSMReportsMessage { SecuritySessionReport = config.SecurityMangerReport });
                else
                    _dialogBase.NotifyError(null, $"Some settings of '{GroupName}' could not be saved. Open the report for details.", title,
                        new OpenSMReportsMessage { SecuritySessionReport = config.SecurityMangerReport });
            }
            catch (OperationCanceledException)
            {
                _dialogBase.NotifyOperationCancelledMsg(title);
                // Cancel and errors clear success. Groups created before the failure stay in
                // created.
                success = false;
            }
            catch (SMException ex)
            {
                _dialogBase.NotifyError(ex, ex.Message, title);
                success = false;
            }
            catch (Exception ex)
            {
                _dialogBase.NotifyError(ex, $"Unable to save the group '{GroupName}'.", title);
                success = false;
            }
            finally
            {
                await _dialogBase.UpdateReport();
                _dialogBase.ShowNotification();
                _dialogBase.OperationCompleted();
            }
            // Publishing and Proceed are skipped only when the run failed and made nothing. A
            // cancel after one site still goes on with that group.
            if (!success && created.Count == 0)
                return;
            // The message carries _parentId so the opener can tell its own refresh request apart.
            _dialogBase.EventAggregator?.PublishOnUIThread(new GroupPermissionsUpdatedMessage { ViewModelId = _parentId });
            // The grant view's own create form stays open: the grant dialog goes on with the new group.
            if (IsFromGrantPermissionView && !IsFromCreateGrpBtn)
            {
                // Only the name and description are cleared. Owner, membership settings and chosen
                // levels carry over to the next group.
                GroupName = GroupDescription = null;
                return;
            }
            // In edit mode created is empty, so the opener gets an empty list.
            _dialogBase.Proceed(created);
        }

        /// <summary>Deletes the edited groups once the user confirms.</summary>
        public async void DeleteGroups()
        {
            // Deleting only applies to edited groups, never to a permissions-only edit.
            if (!IsEditMode || IsPermissionsOnly)
                return;
            // The prompt lists every edited group's name in quotes, separated by commas.
            var confirm = new WPF.App.Dialogs.ConfirmDialogViewModel(SKConstant.Confirm, $"Delete the group(s) {string.Join(", ", UserActionsDataGrid.OfType<SMGroup>().Select(g => "'" + g.Name + "'"))}? Their permissions go with them.", 80);
            // When DialogManager is null, no confirmation is asked and the deletion goes ahead.
            if (_dialogBase.DialogManager != null && await _dialogBase.DialogManager.ShowModalPopup(confirm, _dialogBase) != MetroDialogManager.MetroDialogResult.Ok)
                return;
            bool success = true;
            try
            {
                _dialogBase.IsBusy = true;
                await _dialogBase.CreateReport(SecurityActionType.DeleteGroup, SecuritySessionType.CustomizePermissions);
                // Groups are bucketed by SiteUrl, giving one DeleteGroups call per site. A false
                // result from any site makes success false without stopping the rest.
                using (var securityManager = _migrationBaseFactory.GetInstance<ISecurityManager>())
                    foreach (var bySite in _roleAssignments.Where(r => r.Member is SMGroup).GroupBy(r => r.SiteUrl))
                        success &= await securityManager.DeleteGroups(_connection, bySite.Key, bySite.Select(r => (SMGroup)r.Member).ToList());
                if (success)
                    _dialogBase.NotifySuccess("The group(s) were deleted.", "Delete Groups");
                else
                    _dialogBase.NotifyError(null, "Some groups could not be deleted.", "Delete Groups");
            }
            catch (Exception ex)
            {
                _dialogBase.NotifyError(ex, "Unable to delete the group(s).", "Delete Groups");
                success = false;
            }
            finally
            {
                await _dialogBase.UpdateReport();
                _dialogBase.ShowNotification();
                _dialogBase.OperationCompleted();
            }
            // The refresh message is published even after a failure, since some groups may already
            // be gone. Proceed runs only on full success.
            _dialogBase.EventAggregator?.PublishOnUIThread(new GroupPermissionsUpdatedMessage { ViewModelId = _parentId });
            if (success)
                _dialogBase.Proceed(null);
        }

        public void CloseDialog()
        {
            _dialogBase.Close();
        }
    }
}
