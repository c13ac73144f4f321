/*
 * One permission row on the groups tab, built from a role assignment, the site or list's
 * unique-permission flag and the list id. It holds the row's selection, expand, search and paging
 * state for the row's users. Each SecurityUser points back to its row and sets CanRemove by
 * scanning rawUsers. The row menu tooltips are computed from the CanEnable flags only when
 * SetBtnTooltips runs.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// One row of the groups tab: a permission in force on the site or list (PermissionInfo: its
    /// member and levels). A SharePoint group row expands to its users (the first ten shown,
    /// rawUsers holding them all); the row's menu offers what the current user may do on the group.
    /// </summary>
    public class SecurityGroup : PropertyChangedBase
    {
        private bool isSelected, isSelectAllChecked, isExpanded, hasMoreUsers, canRemove, canEditPermissions, canEnableUsersLstView;
        private bool canEnableAddPermission, canEnableGrpSettings, canEnableViewPermission, isSearchEnabled, hasItems, isMenuButtonChecked;
        private string message, editPrmsnTooltip, userSearchText, viewMoreBtnName = "ViewMore";
        private string addUserTooltip, groupSettingsTooltip, viewPermissionTooltip, removeUserTooltip;
        /// <summary>
        /// Stays null until a load sets Users, so HasItems starts false.
        /// </summary>
        private BindableCollection<SecurityUser> users;

        public SecurityGroup(SKMRoleAssignment permissionInfo, bool hasUniquePermission, string listId)
        {
            PermissionInfo = permissionInfo;
            ListId = listId;
            // True only when Member's PrincipalType is SharePointGroup; a null Member gives false.
            IsGroup = permissionInfo.Member?.PrincipalType == PrincipalType.SharePointGroup;
            // Null unless Member is an SMGroup.
            OwnerTitle = (permissionInfo.Member as SMGroup)?.OwnerTitle;
            // Rows can be checked (for edit or remove) only where the permissions are the site's own.
            CanVisibleCB = hasUniquePermission;
            CanEditPermissions = hasUniquePermission;
            // Every CanEnable flag is still false at this point, so each tooltip gets its denial
            // text. Once the flags are set, SetBtnTooltips must run again, because the flag
            // setters do not update the tooltips.
            SetBtnTooltips(listId);
        }

        public SKMRoleAssignment PermissionInfo { get; }
        public string ListId { get; }
        public bool IsGroup { get; }
        public string OwnerTitle { get; }
        /// <summary>
        /// Null when the assignment has no Member.
        /// </summary>
        public string GroupName => PermissionInfo.Member?.Name;
        public bool CanVisibleCB { get; }
        /// <summary>
        /// SecurityUser.IsSelected looks only in this list to set CanRemove, so a user who is not
        /// in it never enables Remove.
        /// </summary>
        public List<SecurityUser> rawUsers { get; set; } = new List<SecurityUser>();

        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); } }
        public bool IsSelectAllChecked { get { return isSelectAllChecked; } set { isSelectAllChecked = value; NotifyOfPropertyChange(() => IsSelectAllChecked); } }
        public bool IsExpanded { get { return isExpanded; } set { isExpanded = value; NotifyOfPropertyChange(() => IsExpanded); } }
        public string Message { get { return message; } set { message = value; NotifyOfPropertyChange(() => Message); } }
        public bool HasMoreUsers { get { return hasMoreUsers; } set { hasMoreUsers = value; NotifyOfPropertyChange(() => HasMoreUsers); } }
        /// <summary>
        /// The setter also recomputes HasItems: null or an empty collection gives false, and one or
        /// more users gives true.
        /// </summary>
        public BindableCollection<SecurityUser> Users { get { return users; } set { users = value; HasItems = value != null && value.Count > 0; NotifyOfPropertyChange(() => Users); } }
        /// <summary>
        /// SecurityUser.IsSelected sets this, to true while any user in rawUsers is selected.
        /// </summary>
        public bool CanRemove { get { return canRemove; } set { canRemove = value; NotifyOfPropertyChange(() => CanRemove); } }
        public bool CanEditPermissions { get { return canEditPermissions; } set { canEditPermissions = value; NotifyOfPropertyChange(() => CanEditPermissions); } }
        public string EditPrmsnTooltip { get { return editPrmsnTooltip; } set { editPrmsnTooltip = value; NotifyOfPropertyChange(() => EditPrmsnTooltip); } }
        public bool CanEnableUsersLstView { get { return canEnableUsersLstView; } set { canEnableUsersLstView = value; NotifyOfPropertyChange(() => CanEnableUsersLstView); } }
        public bool CanEnableAddPermission { get { return canEnableAddPermission; } set { canEnableAddPermission = value; NotifyOfPropertyChange(() => CanEnableAddPermission); } }
        public bool CanEnableGrpSettings { get { return canEnableGrpSettings; } set { canEnableGrpSettings = value; NotifyOfPropertyChange(() => CanEnableGrpSettings); } }
        public bool CanEnableViewPermission { get { return canEnableViewPermission; } set { canEnableViewPermission = value; NotifyOfPropertyChange(() => CanEnableViewPermission); } }
        public bool IsSearchEnabled { get { return isSearchEnabled; } set { isSearchEnabled = value; NotifyOfPropertyChange(() => IsSearchEnabled); } }
        public string UserSearchText { get { return userSearchText; } set { userSearchText = value; NotifyOfPropertyChange(() => UserSearchText); } }
        public bool HasItems { get { return hasItems; } set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        public string ViewMoreBtnName { get { return viewMoreBtnName; } set { viewMoreBtnName = value; NotifyOfPropertyChange(() => ViewMoreBtnName); } }
        public bool IsMenuButtonChecked { get { return isMenuButtonChecked; } set { isMenuButtonChecked = value; NotifyOfPropertyChange(() => IsMenuButtonChecked); } }
        public string AddUserTooltip { get { return addUserTooltip; } set { addUserTooltip = value; NotifyOfPropertyChange(() => AddUserTooltip); } }
        public string GroupSettingsTooltip { get { return groupSettingsTooltip; } set { groupSettingsTooltip = value; NotifyOfPropertyChange(() => GroupSettingsTooltip); } }
        public string ViewPermissionTooltip { get { return viewPermissionTooltip; } set { viewPermissionTooltip = value; NotifyOfPropertyChange(() => ViewPermissionTooltip); } }
        public string RemoveUserTooltip { get { return removeUserTooltip; } set { removeUserTooltip = value; NotifyOfPropertyChange(() => RemoveUserTooltip); } }

        /// <summary>The row menu's tooltips follow what the current user may do on the group (read by GetCurrentUserPermissionsOnGroup).</summary>
        public void SetBtnTooltips(string listId)
        {
            // An empty or null listId means "site"; any other id means "list/library".
            string scope = string.IsNullOrEmpty(listId) ? "site" : "list/library";
            AddUserTooltip = CanEnableAddPermission ? "Add users to this group" : "You do not have permission to edit the membership of this group";
            GroupSettingsTooltip = CanEnableGrpSettings ? "Change the settings of this group" : "You do not have permission to manage this group";
            ViewPermissionTooltip = CanEnableViewPermission ? "View the permissions of this group" : "You do not have permission to view the membership of this group";
            // This text follows CanEnableUsersLstView, not CanRemove.
            RemoveUserTooltip = CanEnableUsersLstView ? "Remove the selected users from this group"
                : string.Format("You can not remove users of this group on this {0}", scope);
        }
    }
}
