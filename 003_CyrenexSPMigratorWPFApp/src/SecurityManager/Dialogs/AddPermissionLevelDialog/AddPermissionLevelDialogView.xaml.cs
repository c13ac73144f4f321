/*
 * Code-behind for the child-window dialog used to add a permission level.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog
{
    /// <summary>
    /// Interaction logic for AddPermissionLevelDialogView.xaml
    /// </summary>
    public partial class AddPermissionLevelDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
       
        public AddPermissionLevelDialogView()
        {
            InitializeComponent();
        }
    }
}
