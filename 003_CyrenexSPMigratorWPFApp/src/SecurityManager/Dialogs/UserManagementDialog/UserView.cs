/*
 * Five user list filters numbered 0 to 4, with display text in Description attributes. AllUsers is
 * 0, the default, and the others select external, administrator, dead or permissionless accounts.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserManagementDialog
{
    public enum UserView
    {
        [Description("All Users")]
        AllUsers,
        [Description("External Users")]
        ExternalUsers,
        [Description("Site Administratiors")]
        SiteAdministrators,
        [Description("Dead Accounts")]
        DeadAccounts,
        [Description("Users without permissions")]
        UsersWithoutPermissions
    }
}
