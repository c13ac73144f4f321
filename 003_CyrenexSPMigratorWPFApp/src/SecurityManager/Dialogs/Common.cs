/*
 * Two enums record which screen or action opened the create-group view model or the
 * grant-permission view model. Each member's number is set explicitly, so its value stays fixed.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    public enum WhereCreateGroupVMFrom
    {
        CreateGroup = 0,
        GroupSettings = 1,
        CreateGroupBtn = 2,
        GrantPermissions = 3,
        QAGrantPermissions = 4,
        ManageGroups = 5,
        CreateGroupFromManageGroups = 6,
        GroupSettingsFromManageGroups = 7,
        UniquePermissionsVM = 8,
        UniquePermissionsVMThroughCreateBtn =9
    }

    public enum WhereGrantPermissionVMFrom
    {
        SiteOrListPermissionsVM = 0,
        GrantPermissionsVM = 1,
        UniquePermissionsVM = 2
    }
}
