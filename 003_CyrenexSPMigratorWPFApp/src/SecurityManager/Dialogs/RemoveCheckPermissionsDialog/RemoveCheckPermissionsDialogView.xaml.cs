/*
 * Code-behind for the remove-permissions dialog, hosted as a MahApps child window.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.RemoveCheckPermissionsDialog
{
    public partial class RemoveCheckPermissionsDialogView : ChildWindow
    {
        public RemoveCheckPermissionsDialogView()
        {
        }
    }
}
