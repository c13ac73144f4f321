/*
 * Four group list filters with display text in Description attributes; AllGroups is 0, the
 * default, and the other three narrow the list by missing users, missing permissions or disabled
 * owners.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ManageGroupsDialog
{
    public enum GroupView
    {
        [Description("All Groups")]
        AllGroups,
        [Description("Groups without Users")]
        GroupswithoutUsers,
        [Description("Groups without Permissions")]
        GroupswithoutPermissions,
        [Description("Groups with disabled Owners")]
        GroupsWithDisabledOwners
    }
}
