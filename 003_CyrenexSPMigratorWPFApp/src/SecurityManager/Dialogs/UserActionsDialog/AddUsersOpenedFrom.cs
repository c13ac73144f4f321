/*
 * Five origins for the add-users dialog, numbered 0 to 4, with CheckPermissions as the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserActionsDialog
{
    public enum AddUsersOpenedFrom
    {
        CheckPermissions,
        ExternalUserPermissions,
        ManageGroups,
        UserMemberhips,
        UserManagement
    }
}
