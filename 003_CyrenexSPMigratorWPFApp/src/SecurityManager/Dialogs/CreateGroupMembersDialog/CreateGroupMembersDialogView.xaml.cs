/*
 * Code-behind for the group members child window; the constructor has an empty body.
 */
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CreateGroupMembersDialog
{
    public partial class CreateGroupMembersDialogView : ChildWindow
    {
        public CreateGroupMembersDialogView()
        {
        }
    }
}
