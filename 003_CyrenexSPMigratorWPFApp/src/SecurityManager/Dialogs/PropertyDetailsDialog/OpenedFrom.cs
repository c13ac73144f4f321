/*
 * Five origins for the property details dialog; ExternalUserPermission is 0, the default.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PropertyDetailsDialog
{
    public enum OpenedFrom
    {
        ExternalUserPermission,
        QACheckPermission,
        SiteSharing,
        ClonePermissions,
        ExternalUsers
    }
}
