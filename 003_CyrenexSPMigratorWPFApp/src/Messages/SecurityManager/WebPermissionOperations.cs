/*
 * Eight web permission operations numbered 0 to 7 in declaration order; inserting a member shifts
 * the integer values of every member after it.
 */
namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    public enum WebPermissionOperations
    {
        CheckPermissions,
        InheritPermissions,
        InheritanceCheck,
        BreakWithPermissions,
        BreakWithOutPermissions,
        GrantPermissions,
        RemovePermissions,
        CheckPermissionsGrant
    }
}
