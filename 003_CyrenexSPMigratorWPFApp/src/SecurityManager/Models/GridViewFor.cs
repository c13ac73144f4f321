/*
 * Thirteen grid kinds numbered 0 to 12 in declaration order, ShareLinks first; adding a member in
 * the middle renumbers every member after it.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    public enum GridViewFor
    {
        ShareLinks,
        AuditReports,
        CheckPermssions,
        ExternalUsers,
        Administrators,
        DeadAccounts,
        UserManagement,
        ManageGroups,
        AccessRequests,
        PermissionsLevels,
        UniquePermissions,
        ExternalUserPermissions,
        UserMemberships
    }
}
