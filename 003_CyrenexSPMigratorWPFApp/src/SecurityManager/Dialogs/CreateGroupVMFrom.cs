/*
 * Twelve origins for the create-group view model, numbered 0 to 11 in declaration order;
 * CreateGroup is 0, so an unset value reads as CreateGroup.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    public enum CreateGroupVMFrom
    {
        CreateGroup,
        GroupSettings,
        CreateGroupBtn,
        GrantPermissions,
        QAGrantPermissions,
        ManageGroups,
        CreateGroupFromManageGroups,
        GroupSettingsFromManageGroups,
        UniquePermissionsVM,
        UniquePermissionsVMThroughCreateBtn,
        UniquePermissionsGroupSettingsVM,
        Groups
    }
}
