/*
 * Four permission-related actions with default values 0 to 3, EditPermission first.
 */
namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    public enum PermissionAction
    {
        EditPermission,
        ViewPermission,
        GroupSettings,
        AddUser
    }
}
