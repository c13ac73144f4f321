/*
 * Three role assignment categories numbered 0 to 2, with UserAndGroups first.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.QACheckPermissionDialog
{
    public enum RoleAssignmentType
    {
        UserAndGroups,
        Groups,
        O365Groups
    }
}
