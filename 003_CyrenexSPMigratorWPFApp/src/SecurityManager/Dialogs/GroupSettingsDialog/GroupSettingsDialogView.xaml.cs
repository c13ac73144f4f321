/*
 * Code-behind for the group-settings dialog's child window; it holds no logic of its own and only
 * derives from ChildWindow.
 */
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.GroupSettingsDialog
{
    /// <summary>
    /// Interaction logic for GroupSettingsDialogView.xaml
    /// </summary>
    public partial class GroupSettingsDialogView : ChildWindow
    {
        public GroupSettingsDialogView()
        {
        }
    }
}
