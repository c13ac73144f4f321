/*
 * Code-behind for the grant-permissions dialog's child window; it holds no logic of its own and
 * only derives from ChildWindow.
 */
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.GrantPermissionsDialog
{
    /// <summary>
    /// Interaction logic for GrantPermissionsDialogView.xaml
    /// </summary>
    public partial class GrantPermissionsDialogView : ChildWindow
    {
        public GrantPermissionsDialogView()
        {
        }
    }
}
