/*
 * Three origins for the edit permissions dialog; QACheckPermissions is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.EditPermissions
{
    public enum EditPermissionsOpenedFrom
    {
        QACheckPermissions,
        ManageGroups,
        SiteManagement
    }
}
