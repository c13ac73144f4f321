/*
 * Member-adding scope: None is 0 and carries no Description attribute, unlike the two folder-user
 * options that follow it.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer
{
    public enum AddUsersAsMembers
    {
        None,
        [Description("Current Folder Users")]
        CurrentFolderUsers,
        [Description("Nested Folders Users")]
        NestedFoldersUsers
    }
}
