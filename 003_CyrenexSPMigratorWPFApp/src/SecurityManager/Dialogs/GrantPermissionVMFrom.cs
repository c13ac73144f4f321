/*
 * Three origins for the grant permission view model; SiteOrListPermissionsVM is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    public enum GrantPermissionVMFrom
    {
        SiteOrListPermissionsVM,
        GrantPermissionsVM,
        UniquePermissionsVM
    }
}
