/*
 * Code-behind for a MahApps child window; constructing it only loads its XAML-defined layout
 * through InitializeComponent.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserActionsDialog
{
    /// <summary>
    /// Interaction logic for UserActionsDialogView.xaml
    /// </summary>
    public partial class UserActionsDialogView : ChildWindow
    {
        public UserActionsDialogView()
        {
            InitializeComponent();
        }
    }
}
