/*
 * Code-behind for the permission levels dialog, a partial class that completes its XAML view and
 * derives from MahApps' ChildWindow.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PermissionLevelsDialog
{
    /// <summary>
    /// Interaction logic for PermissionLevelsDialogView.xaml
    /// </summary>
    public partial class PermissionLevelsDialogView : ChildWindow
    {
        public PermissionLevelsDialogView()
        {
        }
    }
}
